/*
 * Loads the method editor's analyte and peak tables into fixed sets of four on-screen rows, keeps
 * the peak table's scroll buttons in step with its current index, allows one choice per radio
 * collection and passes drag requests on to a shared touch helper. Both fill methods read
 * AnalyteTableItems or PeakTableItems from AnalyteTableCurrentIndex or PeakTableCurrentIndex
 * onward, and they raise IgnoreAnalysisInputFieldOnTextChanged while they write to the views. The
 * peak scroll handlers change PeakTableCurrentIndex first and then call FillTablePeaks, so the
 * rows are redrawn for the new index. The three radio handlers uncheck every other button of their
 * collection and call ValidateMethod unless MethodLoading is set; the analytes handler also shows
 * or hides the first analyte's solution and concentration rows.
 */
namespace com.calnoren.pstouch
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Util;
    using Android.Widget;
    using CalnoRen;
    using System;
    using Android.Content.Res;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using AndroidX.RecyclerView.Widget;

    public partial class MethodEditorActivity : Activity, MethodEditorDynamicallyGeneratedFields.IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        #region Analyte table

        #region Analyte table

        /// <summary>
        /// Shows up to four analytes, starting at AnalyteTableCurrentIndex, in four fixed row
        /// blocks: row n shows item AnalyteTableCurrentIndex + n - 1 under the label "Analyte " +
        /// (AnalyteTableCurrentIndex + n). For example, with the index at 4 the rows read Analyte 5
        /// to Analyte 8 and take items 4 to 7. Row 1 is always written. Rows 2, 3 and 4 are written
        /// only when the layouts analyte1, analyte2 and analyte3 respectively are not Gone, so a
        /// skipped row keeps whatever it showed last. AnalyteTableItems needs an entry, which may
        /// be null, at every index a reached row reads.
        /// </summary>
        public void FillTableAnalytes()
        {
            // Raised before the first Text assignment and lowered only at the end of the method,
            // so every programmatic write below, including clearing fields to empty, happens while
            // the flag is true.
            IgnoreAnalysisInputFieldOnTextChanged = true;

            //First Analyte
            if (AnalyteTableItems[AnalyteTableCurrentIndex] != null)
            {
                // The label is set the same way in both branches, so an empty slot still shows its
                // position number.
                FindViewById<TextView>(Resource.Id.tbAnalyte1).Text = "Analyte " + (AnalyteTableCurrentIndex + 1).ToString();
                // A present item fills all seven fields from its string properties. Enabled is not
                // touched here, so fields disabled by an earlier pass over an empty slot stay
                // disabled until other code enables them.
                FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Name;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].SolutionNumber;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Concentration;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Step1;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Step2;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Step3;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_1).Text = AnalyteTableItems[AnalyteTableCurrentIndex].Step4;
            }
            else
            {
                // Empty slot: all seven fields are blanked, so values from the item shown before
                // paging do not stay on screen.
                FindViewById<TextView>(Resource.Id.tbAnalyte1).Text = "Analyte " + (AnalyteTableCurrentIndex + 1).ToString();
                FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_1).Text = "";

                // For an empty slot, only the name field is enabled in row 1; solution number,
                // concentration and the four step fields are disabled. Rows 2 to 4 disable the
                // same six fields but leave the name field's Enabled as it was.
                FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt1).Enabled = true;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_1).Enabled = false;
            }

            //First Analyte
            if (FindViewById<LinearLayout>(Resource.Id.analyte1).Visibility != Android.Views.ViewStates.Gone)
            {
                //Second Analyte
                FindViewById<TextView>(Resource.Id.tbAnalyte2).Text = "Analyte " + (AnalyteTableCurrentIndex + 2).ToString();
                // This line runs whenever analyte1 is not Gone, so the collection must have an
                // entry at AnalyteTableCurrentIndex + 1. A null entry there means an empty slot.
                if (AnalyteTableItems[AnalyteTableCurrentIndex + 1] != null)
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].SolutionNumber;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Concentration;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Step1;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Step2;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Step3;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_2).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 1].Step4;
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_2).Enabled = false;
                }
            }
            //Second Analyte
            if (FindViewById<LinearLayout>(Resource.Id.analyte2).Visibility != Android.Views.ViewStates.Gone)
            {
                // Third Analyte
                FindViewById<TextView>(Resource.Id.tbAnalyte3).Text = "Analyte " + (AnalyteTableCurrentIndex + 3).ToString();
                // This check depends only on analyte2, not on the one above, so this row can be
                // refreshed even when row 2 was skipped. It reads AnalyteTableCurrentIndex + 2.
                if (AnalyteTableItems[AnalyteTableCurrentIndex + 2] != null)
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].SolutionNumber;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Concentration;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Step1;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Step2;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Step3;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_3).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 2].Step4;
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_3).Enabled = false;
                }
            }

            //Third Analyte
            if (FindViewById<LinearLayout>(Resource.Id.analyte3).Visibility != Android.Views.ViewStates.Gone)
            {
                // Fourth Analyte
                FindViewById<TextView>(Resource.Id.tbAnalyte4).Text = "Analyte " + (AnalyteTableCurrentIndex + 4).ToString();
                // The fourth row follows the same pattern. It is gated by analyte3 and reads
                // AnalyteTableCurrentIndex + 3, the furthest index this method touches.
                if (AnalyteTableItems[AnalyteTableCurrentIndex + 3] != null)
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].SolutionNumber;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Concentration;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Step1;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Step2;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Step3;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_4).Text = AnalyteTableItems[AnalyteTableCurrentIndex + 3].Step4;
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethAnalyt4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethSlNr4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethConcen4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep1_4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep2_4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep3_4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethStep4_4).Enabled = false;
                }
            }
            // Lowered once all rows are written. Nothing in between returns early, so this is
            // reached after a full pass.
            IgnoreAnalysisInputFieldOnTextChanged = false;
        }

        #endregion


        #region Peak table

        /// <summary>
        /// Handles touches on the peak table's left scroll button. On Down it shows the pressed
        /// drawable; on Up it restores the normal drawable and steps one peak back. Other actions,
        /// such as Move, change nothing. sender is cast to LinearLayout, so the handler must only
        /// be attached to a LinearLayout.
        /// </summary>
        private void TablePeaksPreviousOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            // The background swap on Down and Up gives press feedback on every press, even when no
            // paging follows.
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonShapePressed);
            }

            // Paging happens on release, not on press, so a tap moves the table once.
            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonShape);

                // Show previous peak
                if (PeakTableCurrentIndex > 0)
                {
                    // The index is lowered before FillTablePeaks runs, because that method reads
                    // PeakTableCurrentIndex to choose which four items to show. At index 0 nothing
                    // changes and the tap only restores the background.
                    PeakTableCurrentIndex--;
                    FillTablePeaks();

                    // After stepping back, the index just left is a later position, so the right
                    // button is shown again. For example, going from index 1 to 0 shows the right
                    // button, and then the check below hides the left one.
                    FindViewById<LinearLayout>(Resource.Id.btnScrollRightPeaks).Visibility = Android.Views.ViewStates.Visible;
                    // Hides the left button once the first position is reached, since a further
                    // tap would fail the index > 0 test.
                    if (PeakTableCurrentIndex == 0)
                    {
                        // Invisible rather than Gone keeps the button's space in the layout, so
                        // nothing around it moves.
                        FindViewById<LinearLayout>(Resource.Id.btnScrollLeftPeaks).Visibility = Android.Views.ViewStates.Invisible;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same as the previous handler for the right scroll button: press feedback on
        /// Down, and on Up one step forward as long as the new index does not pass
        /// PeakTableCurrentIndexMax.
        /// </summary>
        private void TablePeaksNextOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonShapePressed);
            }

            if (touchEventArgs.Event.Action == MotionEventActions.Up)
            {
                ((LinearLayout)sender).SetBackgroundResource(Resource.Drawable.buttonShape);

                // Show next peak
                if (PeakTableCurrentIndex + 1 <= PeakTableCurrentIndexMax)
                {
                    // For example, with PeakTableCurrentIndexMax at 3 and the index at 2, the test
                    // 3 <= 3 passes, the index becomes 3 and the right button is hidden below. A
                    // further tap fails the test, since 4 > 3, and only resets the background.
                    PeakTableCurrentIndex++;
                    // FillTablePeaks reads up to PeakTableCurrentIndex + 3. At the maximum index,
                    // PeakTableItems must therefore still have entries up to
                    // PeakTableCurrentIndexMax + 3 for every row that is not skipped.
                    FillTablePeaks();

                    // Moving forward always leaves an earlier position behind, so the left button
                    // is made visible.
                    FindViewById<LinearLayout>(Resource.Id.btnScrollLeftPeaks).Visibility = Android.Views.ViewStates.Visible;
                    // Hides the right button at PeakTableCurrentIndexMax, since the next tap would
                    // fail the test above.
                    if (PeakTableCurrentIndex == PeakTableCurrentIndexMax)
                    {
                        FindViewById<LinearLayout>(Resource.Id.btnScrollRightPeaks).Visibility = Android.Views.ViewStates.Invisible;
                    }
                }
            }
        }
        /// <summary>
        /// Shows up to four peaks starting at PeakTableCurrentIndex, with the same row gating as
        /// FillTableAnalytes: row 1 always, and rows 2 to 4 only when the layouts Peak1, Peak2 and
        /// Peak3 respectively are not Gone. Each row has five controls: name, peak value, Auto
        /// checkbox, and left and right edge fields. Unlike the analyte rows, these rows have no
        /// position label.
        /// </summary>
        public void FillTablePeaks()
        {
            // Raised for the whole fill and lowered at the end, as in FillTableAnalytes.
            IgnoreAnalysisInputFieldOnTextChanged = true;
            //First Analyte
            if (PeakTableItems[PeakTableCurrentIndex] != null)
            {
                // A present item first enables all five controls, which undoes any disabling left
                // by an earlier empty slot at this position. The Auto branch below may then
                // disable the edge fields again.
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt1).Enabled = true;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak1).Enabled = true;
                FindViewById<CheckBox>(Resource.Id.csPeak1).Enabled = true;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Enabled = true;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Enabled = true;
                // Name and EPeak are shown for a present item whatever Auto is.
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt1).Text = PeakTableItems[PeakTableCurrentIndex].Name;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak1).Text = PeakTableItems[PeakTableCurrentIndex].EPeak;
                // The checkbox mirrors Auto. Assigning Checked also fires the box's checked-change
                // listeners, if any, when the value changes, and this happens while the
                // text-change flag is set.
                FindViewById<CheckBox>(Resource.Id.csPeak1).Checked = PeakTableItems[PeakTableCurrentIndex].Auto;
                // With Auto off, the stored ELeft and ERight are shown and editable. With Auto on,
                // both edge fields are blanked and disabled, so a checked box always goes with
                // empty, locked edges.
                if (!PeakTableItems[PeakTableCurrentIndex].Auto)
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Text = PeakTableItems[PeakTableCurrentIndex].ELeft;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Text = PeakTableItems[PeakTableCurrentIndex].ERight;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Enabled = true;
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Enabled = false;
                }
            }
            else
            {
                // Empty slot: every field is blanked, the box is checked to match the blank edge
                // fields, and all five controls are disabled so nothing can be entered at a
                // position that has no item. Unlike the analyte table, the name field is disabled
                // too.
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak1).Text = "";
                FindViewById<CheckBox>(Resource.Id.csPeak1).Checked = true;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Text = "";
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak1).Enabled = false;
                FindViewById<CheckBox>(Resource.Id.csPeak1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE1).Enabled = false;
                FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE1).Enabled = false;
            }
            //First Peak
            if (FindViewById<LinearLayout>(Resource.Id.Peak1).Visibility != Android.Views.ViewStates.Gone)
            {
                // Second Peak                
                if (PeakTableItems[PeakTableCurrentIndex + 1] != null)
                {
                    // Same handling as row 1, for item PeakTableCurrentIndex + 1. This read needs
                    // the collection to have that index whenever Peak1 is not Gone.
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt2).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak2).Enabled = true;
                    FindViewById<CheckBox>(Resource.Id.csPeak2).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt2).Text = PeakTableItems[PeakTableCurrentIndex + 1].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak2).Text = PeakTableItems[PeakTableCurrentIndex + 1].EPeak;
                    FindViewById<CheckBox>(Resource.Id.csPeak2).Checked = PeakTableItems[PeakTableCurrentIndex + 1].Auto;
                    if (!PeakTableItems[PeakTableCurrentIndex + 1].Auto)
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Text = PeakTableItems[PeakTableCurrentIndex + 1].ELeft;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Text = PeakTableItems[PeakTableCurrentIndex + 1].ERight;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Enabled = true;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Enabled = true;
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Enabled = false;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Enabled = false;
                    }
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak2).Text = "";
                    FindViewById<CheckBox>(Resource.Id.csPeak2).Checked = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak2).Enabled = false;
                    FindViewById<CheckBox>(Resource.Id.csPeak2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE2).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE2).Enabled = false;
                }
            }
            //Second Peak
            if (FindViewById<LinearLayout>(Resource.Id.Peak2).Visibility != Android.Views.ViewStates.Gone)
            {
                // Third Peak
                if (PeakTableItems[PeakTableCurrentIndex + 2] != null)
                {
                    // The third row reads PeakTableCurrentIndex + 2 and depends only on Peak2, not
                    // on whether row 2 was written.
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt3).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak3).Enabled = true;
                    FindViewById<CheckBox>(Resource.Id.csPeak3).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt3).Text = PeakTableItems[PeakTableCurrentIndex + 2].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak3).Text = PeakTableItems[PeakTableCurrentIndex + 2].EPeak;
                    FindViewById<CheckBox>(Resource.Id.csPeak3).Checked = PeakTableItems[PeakTableCurrentIndex + 2].Auto;
                    if (!PeakTableItems[PeakTableCurrentIndex + 2].Auto)
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Text = PeakTableItems[PeakTableCurrentIndex + 2].ELeft;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Text = PeakTableItems[PeakTableCurrentIndex + 2].ERight;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Enabled = true;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Enabled = true;
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Enabled = false;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Enabled = false;
                    }
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak3).Text = "";
                    FindViewById<CheckBox>(Resource.Id.csPeak3).Checked = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak3).Enabled = false;
                    FindViewById<CheckBox>(Resource.Id.csPeak3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE3).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE3).Enabled = false;
                }
            }
            //Third Peak
            if (FindViewById<LinearLayout>(Resource.Id.Peak3).Visibility != Android.Views.ViewStates.Gone)
            {
                // Fourth Peak
                if (PeakTableItems[PeakTableCurrentIndex + 3] != null)
                {
                    // The fourth row reads PeakTableCurrentIndex + 3, the furthest index
                    // FillTablePeaks touches, and is gated by Peak3.
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt4).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak4).Enabled = true;
                    FindViewById<CheckBox>(Resource.Id.csPeak4).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Enabled = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt4).Text = PeakTableItems[PeakTableCurrentIndex + 3].Name;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak4).Text = PeakTableItems[PeakTableCurrentIndex + 3].EPeak;
                    FindViewById<CheckBox>(Resource.Id.csPeak4).Checked = PeakTableItems[PeakTableCurrentIndex + 3].Auto;
                    if (!PeakTableItems[PeakTableCurrentIndex + 3].Auto)
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Text = PeakTableItems[PeakTableCurrentIndex + 3].ELeft;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Text = PeakTableItems[PeakTableCurrentIndex + 3].ERight;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Enabled = true;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Enabled = true;
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Text = "";
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Enabled = false;
                        FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Enabled = false;
                    }
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak4).Text = "";
                    FindViewById<CheckBox>(Resource.Id.csPeak4).Checked = true;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Text = "";
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeakAnalyt4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethPeak4).Enabled = false;
                    FindViewById<CheckBox>(Resource.Id.csPeak4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethLeftE4).Enabled = false;
                    FindViewById<TextView>(Resource.Id.tbMuxDetMethRightE4).Enabled = false;
                }
            }
            // Lowered after the last row, matching the raise at the top.
            IgnoreAnalysisInputFieldOnTextChanged = false;
        }
        #endregion

        #endregion

        /// <summary>
        /// Allows at most one button of RadioGroupDetermination to stay checked: when one is
        /// checked, every other button in the collection is unchecked.
        /// </summary>
        private void ProcessDeterminationRadioButtonClick(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            // Only a check runs the body; an uncheck, including one made by the loop below,
            // returns at once. If the other buttons share this handler, the loop re-enters it only
            // with IsChecked false, so the calls do not cascade.
            if (args.IsChecked)
            {
                foreach (RadioButton radio in RadioGroupDetermination)
                {
                    // The sender is skipped so the button just checked stays checked. The cast
                    // throws if sender is not a RadioButton.
                    if (radio != (RadioButton)sender)
                    {
                        radio.Checked = false;
                    }
                }

                // ValidateMethod is skipped while MethodLoading is set, so checked changes made
                // during a load do not each call it. Outside loading, every new selection calls
                // ValidateMethod.
                if (!MethodLoading)
                {
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// Applies the same single-choice rule to RadioGroupAnalytes, plus a layout change that
        /// depends on which button was checked.
        /// </summary>
        private void ProcessAnalytesRadioButtonClick(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (args.IsChecked)
            {
                foreach (RadioButton radio in RadioGroupAnalytes)
                {
                    if (radio != (RadioButton)sender)
                    {
                        radio.Checked = false;
                    }
                }

                // The sender is compared with the buttons looked up by id. A sender that is
                // neither rbtnNormalDetermination nor rbtnStandardAddition changes no layout, but
                // it still unchecks the others and is validated.
                if (sender == FindViewById<RadioButton>(Resource.Id.rbtnNormalDetermination))
                {
                    // Normal determination shows the first analyte's solution number and
                    // concentration rows and puts the text µl into the four text views textView29
                    // to textView32.
                    FindViewById<TableRow>(Resource.Id.tbMuxDetMethSlNr1Row).Visibility = Android.Views.ViewStates.Visible;
                    FindViewById<TableRow>(Resource.Id.tbMuxDetMethConcen1Row).Visibility = Android.Views.ViewStates.Visible;
                    FindViewById<TextView>(Resource.Id.textView29).Text = "µl";
                    FindViewById<TextView>(Resource.Id.textView30).Text = "µl";
                    FindViewById<TextView>(Resource.Id.textView31).Text = "µl";
                    FindViewById<TextView>(Resource.Id.textView32).Text = "µl";
                }
                else if (sender == FindViewById<RadioButton>(Resource.Id.rbtnStandardAddition))
                {
                    // Standard addition removes both rows with Gone, so they take no space, and
                    // blanks the four text views. FillTableAnalytes still writes to the fields
                    // inside these rows; they are only hidden.
                    FindViewById<TableRow>(Resource.Id.tbMuxDetMethSlNr1Row).Visibility = Android.Views.ViewStates.Gone;
                    FindViewById<TableRow>(Resource.Id.tbMuxDetMethConcen1Row).Visibility = Android.Views.ViewStates.Gone;
                    FindViewById<TextView>(Resource.Id.textView29).Text = "";
                    FindViewById<TextView>(Resource.Id.textView30).Text = "";
                    FindViewById<TextView>(Resource.Id.textView31).Text = "";
                    FindViewById<TextView>(Resource.Id.textView32).Text = "";
                }


                // Runs after the visibility change above and, as in the other handlers, not while
                // MethodLoading is set.
                if (!MethodLoading)
                {
                    ValidateMethod();
                }
            }
        }

        /// <summary>
        /// Applies the same single-choice rule and validation to RadioGroupPeaks, with no layout
        /// change.
        /// </summary>
        private void ProcessPeaksRadioButtonClick(object sender, CompoundButton.CheckedChangeEventArgs args)
        {
            if (args.IsChecked)
            {
                foreach (RadioButton radio in RadioGroupPeaks)
                {
                    if (radio != (RadioButton)sender)
                    {
                        radio.Checked = false;
                    }
                }

                if (!MethodLoading)
                {
                    ValidateMethod();
                }
            }
        }

        // IOnStartDragListener Methods
        public void OnStartDrag(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder)
        {
            // The helper is reached through the type name MethodEditorDynamicallyGeneratedFields.
            // While it is null, a drag request is dropped without error.
            if (MethodEditorDynamicallyGeneratedFields.MixedModeItemTouchHelper != null)
            {
                // The holder is passed on unchanged, and the helper decides how the drag proceeds.
                MethodEditorDynamicallyGeneratedFields.MixedModeItemTouchHelper.StartDrag(viewHolder);
            }
        }
    }
}
