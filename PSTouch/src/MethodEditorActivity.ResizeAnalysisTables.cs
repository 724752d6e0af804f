/*
 * Works out how many columns of the analysis tables and the peak tables fit on the current screen,
 * shows or hides the matching views, and sets the scroll limits and arrows for the analysis table.
 * It counts columns from the display width in pixels, with a minimum of three. Everything is
 * hidden first and then shown again by threshold, so the result depends only on the new count and
 * not on what was visible before. It also holds a helper that turns all analysis-setting inputs on
 * or off together, and a check on technique ids.
 */
using Android.App;
using Android.Widget;
using Android.Views;
using static com.calnoren.pstouch.MethodEditorDynamicallyGeneratedFields;

namespace com.calnoren.pstouch
{    
    public partial class MethodEditorActivity : Activity, IInputContainer, RowItemTouchHelper.IOnStartDragListener
    {
        /// <summary>
        /// Recomputes the visible column counts and view states. It reads AnalysisTablesColumns and
        /// PeakTablesColumns as totals at the start, then overwrites them with the visible counts
        /// at the end. It also sets AnalyteTableCurrentIndexMax and PeakTableCurrentIndexMax and
        /// keeps the two current indexes inside them. It brackets the visibility changes with the
        /// soft-keyboard ignore flag.
        /// </summary>
        private void ResizeAnalysisTables()
        {
            // The totals are set back to 6 and 5 on every call because the end of this method
            // stores the visible counts in these same fields. Without this reset, each call would
            // clamp against the previous call's smaller result, and the column count could only
            // shrink.
            AnalysisTablesColumns = 6;
            PeakTablesColumns = 5;

            var display = WindowManager.DefaultDisplay;

            Android.Graphics.Point sizePoint = new Android.Graphics.Point();
            // GetSize fills the point with the default display's width and height in pixels. Only
            // the width is used.
            display.GetSize(sizePoint);
            int screenwidth = sizePoint.X;

            int AnalysisColumnsShown = 0;
            int PeakTableColumnsShown = 0;

            // Each analysis column is budgeted 115 units, and 20 units of the width are set aside
            // for the table itself. Both are multiplied by the same DPI scale factor below.
            int AnalysisInputWidth = 115;
            int TableWidth = 20;

            // The layout mode is read from the Tag of a view in the main activity, not in this
            // one. A tag of "normal" lets the columns use the full width. Any other tag limits
            // them to 65 percent of the width.
            if (AppSession.MainActivity.FindViewById(Resource.Id.tblAnalysisSettings).Tag.ToString() == "normal")
            {
                // The scale factor multiplies every term, so it cancels out and the count is
                // floor((width − 20) / 115). For example, a width of 1080 gives floor(1060 / 115)
                // = floor(9.2) = 9. The clamp further down then cuts this to 6.
                AnalysisColumnsShown = System.Convert.ToInt32(System.Math.Floor(((screenwidth * AppSession.DPIScaleFactor) - (TableWidth * AppSession.DPIScaleFactor)) / (AnalysisInputWidth * AppSession.DPIScaleFactor)));
            }
            else
            {
                // Same formula, but only 65 percent of the width is used. For example, a width of
                // 1080 gives floor(1060 × 0.65 / 115) = floor(5.99) = 5 columns, and 720 gives
                // floor(455 / 115) = 3.
                AnalysisColumnsShown = System.Convert.ToInt32(System.Math.Floor(((screenwidth * AppSession.DPIScaleFactor) - (TableWidth * AppSession.DPIScaleFactor)) * .65 / (AnalysisInputWidth * AppSession.DPIScaleFactor)));
            }

            //make at least 3 columns
            if (AnalysisColumnsShown < 3)
            {
                // The floor of three means the column-2 views further down are always shown.
                // Narrow screens still get columns 0 through 2 and reach the rest by scrolling.
                AnalysisColumnsShown = 3;
            }

            // The peak count is copied before the analysis clamp, so each table is capped against
            // its own total. For example, 9 becomes 6 analysis columns and 5 peak columns.
            PeakTableColumnsShown = AnalysisColumnsShown;

            // The count can't go over the number of columns the table has. Because of the reset at
            // the top, that cap is 6 here.
            if (AnalysisColumnsShown > AnalysisTablesColumns)
            {
                AnalysisColumnsShown = AnalysisTablesColumns;
            }

            if (PeakTableColumnsShown > PeakTablesColumns)
            {
                PeakTableColumnsShown = PeakTablesColumns;
            }

            // Hiding views that may hold focus can move focus between inputs. The flag is raised
            // before any visibility change and lowered at the end, so the soft-keyboard helper can
            // treat those focus changes as layout noise rather than user input.
            AppSession.SoftKeyboard.IgnoreFocusChangeAnaysisInput = true;

            //Analysis table arrows
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisArrowRight).Visibility = ViewStates.Gone;
            // Both arrows start hidden. They are shown again only after the scroll index has been
            // clamped, near the end of the method.
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisArrowLeft).Visibility = ViewStates.Gone;

            //Analysis table columns
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter2Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter3Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter4Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter5Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis5Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter5Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration5Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter5Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear5Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter5Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank5Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter4Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter4Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter4Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter3Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter3Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter3Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter2Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter2Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter2Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank2Input).Visibility = ViewStates.Gone;

            // Column n (analysis, calibration, clear and blank rows, each with a header and an
            // input) is shown when more than n columns fit. Since every optional column was hidden
            // just above, a smaller count after a resize leaves the higher columns hidden. Columns
            // 0 and 1 are not touched here.
            if (AnalysisColumnsShown > 5)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter5Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis5Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter5Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration5Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter5Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear5Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter5Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank5Input).Visibility = ViewStates.Visible;
            }

            // With 5 columns shown, columns 2 to 4 are visible and column 5 stays hidden.
            if (AnalysisColumnsShown > 4)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter4Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter4Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter4Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter4Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank4Input).Visibility = ViewStates.Visible;
            }

            // With 4 columns shown, columns 2 and 3 are visible.
            if (AnalysisColumnsShown > 3)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter3Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter3Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter3Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter3Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank3Input).Visibility = ViewStates.Visible;
            }

            // This is always true, because the count is at least 3 by this point.
            if (AnalysisColumnsShown > 2)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisFilter2Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Analysis2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_CalibrationFilter2Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Calibration2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_ClearFilter2Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Clear2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_BlankFilter2Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Blank2Input).Visibility = ViewStates.Visible;
            }

            //Peak table columns
            FindViewById<TableRow>(Resource.Id.TableRow_Title1).Visibility = ViewStates.Gone;
            // The peak title row and its three titles are hidden together with peak columns 1 to
            // 4. The title row is then shown again only for narrower layouts, further down.
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle0).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle1).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle2).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter4Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth4Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter3Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth3Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter2Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth2Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter1Header).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak1Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight1Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea1Input).Visibility = ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth1Input).Visibility = ViewStates.Gone;

            // The peak table uses the same rule: column n (header, input, height, area and width)
            // is shown when the count is greater than n. The count here is 3 to 5, so 3 shows
            // columns 1 and 2, and 5 shows columns 1 to 4.
            if (PeakTableColumnsShown > 4)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter4Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea4Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth4Input).Visibility = ViewStates.Visible;
            }

            if (PeakTableColumnsShown > 3)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter3Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea3Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth3Input).Visibility = ViewStates.Visible;
            }

            if (PeakTableColumnsShown > 2)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter2Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea2Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth2Input).Visibility = ViewStates.Visible;
            }

            // This is always true, because the peak count is at least 3.
            if (PeakTableColumnsShown > 1)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakFilter1Header).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_Peak1Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakHeight1Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakArea1Input).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakWidth1Input).Visibility = ViewStates.Visible;
            }

            // The title row appears only when fewer than five peak columns fit, which means a
            // count of 3 or 4. For example, a count of 4 shows the row with PeakTitle0 and
            // PeakTitle1. A count of 3 shows only PeakTitle0. A count of 5 leaves the whole row
            // hidden.
            if (PeakTableColumnsShown - 1 < 4)
            {
                FindViewById<TableRow>(Resource.Id.TableRow_Title1).Visibility = ViewStates.Visible;

                // At least 3 peak columns are always shown, so PeakTitle0 is visible whenever the
                // row is.
                if (PeakTableColumnsShown > 2)
                {
                    FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle0).Visibility = ViewStates.Visible;
                }

                if (PeakTableColumnsShown > 3)
                {
                    FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle1).Visibility = ViewStates.Visible;
                }

                if (PeakTableColumnsShown > 4)
                {
                    FindViewById<LinearLayout>(Resource.Id.LinearLayout_PeakTitle2).Visibility = ViewStates.Visible;
                }
            }

            // This is the furthest the analysis table can scroll, measured in columns. With 6
            // columns in total and 4 shown, the maximum index is 2.
            AnalyteTableCurrentIndexMax = AnalysisTablesColumns - AnalysisColumnsShown;

            // This keeps the maximum at zero or above. After the clamp, the shown count is at most
            // 6, so it would otherwise be 6 − shown.
            AnalyteTableCurrentIndexMax = AnalyteTableCurrentIndexMax < 0 ? 0 : AnalyteTableCurrentIndexMax;

            // The peak table uses the same scroll limit: 5 minus the shown count. For example, 3
            // shown gives a maximum of 2.
            PeakTableCurrentIndexMax = PeakTablesColumns - PeakTableColumnsShown;

            PeakTableCurrentIndexMax = PeakTableCurrentIndexMax < 0 ? 0 : PeakTableCurrentIndexMax;

            // If the screen now fits more columns, the old index may point past the new maximum.
            // Pulling it back keeps the last column flush with the edge instead of showing empty
            // space.
            if (AnalyteTableCurrentIndex > AnalyteTableCurrentIndexMax)
            {
                AnalyteTableCurrentIndex = AnalyteTableCurrentIndexMax;
            }

            if (PeakTableCurrentIndex > PeakTableCurrentIndexMax)
            {
                PeakTableCurrentIndex = PeakTableCurrentIndexMax;
            }

            // The right arrow appears only while there are hidden columns to the right. For
            // example, with a maximum of 2, indexes 0 and 1 show it and index 2 does not.
            if (AnalyteTableCurrentIndexMax > 0 && AnalyteTableCurrentIndex < AnalyteTableCurrentIndexMax)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisArrowRight).Visibility = ViewStates.Visible;
            }

            // The left arrow appears whenever the table has been scrolled off its first column.
            // Both arrows can be visible at once.
            if (AnalyteTableCurrentIndex > 0)
            {
                FindViewById<LinearLayout>(Resource.Id.LinearLayout_AnalysisArrowLeft).Visibility = ViewStates.Visible;
            }

            // From here on, these two fields hold the visible counts, not the totals. Code that
            // reads them between calls sees how many columns are on screen. The next call resets
            // them to 6 and 5 before computing again.
            AnalysisTablesColumns = AnalysisColumnsShown;
            PeakTablesColumns = PeakTableColumnsShown;
            // The visibility changes are done, so focus changes are handled normally again.
            AppSession.SoftKeyboard.IgnoreFocusChangeAnaysisInput = false;
        }

        /// <summary>
        /// Sets the Enabled state of all analysis-setting controls at once to the given value. This
        /// covers the baseline-algorithm radio buttons and the parameter fields for each algorithm,
        /// the polynomial-order spinner, the smoothing and lambda edits, and the primary-peak
        /// selector. It also covers the from/to, expect, width and limit fields for each peak
        /// search mode, and the start percentage. Values are left unchanged; only whether the user
        /// can edit them changes.
        /// </summary>
        public void ToggleAnalysisSettingsInputsEnabled(bool enabled)
        {
            FindViewById<RadioButton>(Resource.Id.rdoBaselineAlgNone).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoBaselineAlgRandlesSevcik).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoBaselineAlgSemiIntegration).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoBaselineAlgLinearSubtraction).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopePre).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopePost).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopePeak).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopeSince).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopeHalfMax).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopeAfter).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtRandlesSlopeLimit).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopePre).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopePost).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopePeak).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopeSince).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopeHalfMax).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopeAfter).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtSemiIntegrationTwinPeakWindowSlopeLimit).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionPre).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionPost).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionPeak).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionSince).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionHalfMax).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionAfter).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionIntersectionLimit).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2Pre).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2Post).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2Peak).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2Since).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2HalfMax).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2After).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtLinearSubtractionS2Limit).Enabled = enabled;

            ((Spinner)FindViewById(Resource.Id.spnAnalysisPolynomalOrder)).Enabled = enabled;
            FindViewById<EditText>(Resource.Id.edtAnalysisSmoothLevels).Enabled = enabled;
            FindViewById<EditText>(Resource.Id.edtTargetBaselineFilterLambda).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoPrimaryPeakSelectorPossitive).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoPrimaryPeakSelectorNo).Enabled = enabled;
            FindViewById<RadioButton>(Resource.Id.rdoPrimaryPeakSelectorNegative).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchPossitiveFrom).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchPossitiveTo).Enabled = enabled;
            FindViewById<CheckBox>(Resource.Id.chkExpectPeakPossitive).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakWidthPossitive).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakLimitPossitive).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtPeakSearchNegativeFrom).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchNegativeTo).Enabled = enabled;
            FindViewById<CheckBox>(Resource.Id.chkExpectPeakNegative).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakWidthNegative).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakLimitNegative).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchUserFrom).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchUserTo).Enabled = enabled;
            FindViewById<CheckBox>(Resource.Id.chkExpectPeakUser).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakWidthUser).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakLimitUser).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchAbsoluteFrom).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakSearchAbsoluteTo).Enabled = enabled;
            FindViewById<CheckBox>(Resource.Id.chkExpectPeakAbsolute).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakWidthAbsolute).Enabled = enabled;
            FindViewById<TextView>(Resource.Id.txtAnalysisPeakLimitAbsolute).Enabled = enabled;
            FindViewById<EditText>(Resource.Id.edtStartPercentage).Enabled = enabled;
        }

        /// <summary>
        /// Returns true only for the ids 0, 1, 2 and 6. Every other value, including negative ones
        /// and ids between these (such as 3, 4 and 5), returns false.
        /// </summary>
        public bool IsAnalyticTechnique(int techniqueId)
        {
            if (techniqueId == 0 || techniqueId == 1 ||
                techniqueId == 2 || techniqueId == 6)
            {
                return true;
            }

            return false;
        }
    }
}
